/*
 * Counter of transaction numbers: the first GetNewNumber call returns 1, and num reports the last
 * number issued, or 0 before any call.
 */
namespace common.Communication.GSAP.Util
{
    public class TransactionNumber
    {
        private uint _num;

        public TransactionNumber()
        {
            this._num = 0;
        }

        public uint GetNewNumber()
        {
            _num++;

            return num;
        }

        public uint num => this._num;
    }
}
