/*
 * Implements a protocol named "Test" on the library's base class: each received buffer is scanned
 * byte by byte, then a two-byte counter is sent back and advanced.
 */
using System;

namespace ExportTest
{
    public class ClassExportGate2 : ExportLib.ClassExportLib2
    {
        public override String ProtocolGetName()
        {
            return "Test";
        }

        public override void ProtocolInit(String option)
        {

        }
        public override void ProtocolUnInit()
        {

        }
        public override void ProtocolRecvBytes(byte[] buf, int size)
        {
            //억지로 CPU사용하게 하기. # 좋은 예제는 아니나 현재 테스트로는 이런 식으로 가야 1쓰레드가 100%이상 사용하니... 예제로 사용
            int test1=0;
            for (int a = 0; a < size; a++)
            {
                test1 = buf[a];
            }

            byte[] testSendData = new byte[100];

            // High byte first, then low byte; for test = 300 this gives 1 and 44.
            testSendData[0] = (byte)(test / 256);
            testSendData[1] = (byte)(test % 256);

            // Only the first two of the 100 bytes are sent.
            SendBytes(testSendData, 2);
            test++;

        }

        public override int ProtocolOption(ref string option)
        {
            return 0;
        }
        /// <summary>
        /// Counts replies across calls, starting at zero.
        /// </summary>
        private int test = 0;
    }
}
