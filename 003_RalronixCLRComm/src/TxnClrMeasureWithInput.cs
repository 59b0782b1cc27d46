/*
 * Extends a measure transaction with a parameter object of the chosen type. The object is appended
 * after the base measure fields on pack and read back in the same order on unpack, so both sides
 * must agree on TInputParms.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    // Measure transaction carrying a set of input parameters
    public class TxnClrMeasure<TInputParms> : TxnClrMeasure
        where TInputParms : MeasureInputParms, new()
    {
        private TInputParms _inputParms = new TInputParms();
        public TxnClrMeasure()
        {
        }
        public override void Init()
        {
            base.Init();
            _inputParms.Init();
        }

        public TInputParms InputParms
        {
            get
            {
                return _inputParms;
            }
        }

        #region Binary packing/unpacking
        public override void PackMainData(BytePacker bp)
        {
            base.PackMainData(bp);
            // Order matters: the parameters follow the base fields in the byte stream.
            _inputParms.Pack(bp);
        }

        // unpack transaction from clr
        public override void UnpackMainData(ByteUnpacker bu)
        {
            base.UnpackMainData(bu);
            _inputParms.Unpack(bu);
        }
        #endregion
    }
}
