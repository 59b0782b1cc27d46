/*
 * Adds an auxiliary data block to a measure transaction that has input parameters. Init builds the
 * block, and its size and packing go through the separate aux hooks rather than the main data.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    public class TxnClrMeasure<TInputParams, TAuxData> : TxnClrMeasure<TInputParams>
        where TInputParams : MeasureInputParms, new()
        where TAuxData : MeasureAuxData, new()
    
    {
        private TAuxData _auxData;

        public TxnClrMeasure()
        { 
        }
        public override void Init()
        {
            base.Init();
            // _auxData is assigned only here, and AuxDataSize and both aux pack hooks read it.
            _auxData = new TAuxData();
            _auxData.Init();
        }

        public TAuxData AuxData
        {
            get
            {
                return _auxData;
            }
        }

        public override int AuxDataSize
        {
            get 
            {
                TAuxData ad = AuxData;
                return ad.ByteSize;
            }
        }


        #region Binary packing/unpacking
        public override void PackAuxData(BytePacker bp)
        {
            TAuxData ad = AuxData;
            ad.Pack(bp);
        }

        // unpack auxiliary data from clr
        public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
        {
            TAuxData ad = AuxData;
            // nAuxSize is handed on so the block can read the length the stream gives.
            ad.Unpack(bu, nAuxSize);
        }
        #endregion
    }

}
