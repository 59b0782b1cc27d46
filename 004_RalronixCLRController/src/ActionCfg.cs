/*
 * ActionCfg builds and keeps a private DspParams object, which has no members beyond its
 * constructor.
 */
namespace Ralronix.CLR.Controller
{
    class ActionCfg
    {
        private DspParams _dspparams;
        public ActionCfg()
        {
            _dspparams = new DspParams();
        }
    }
    class DspParams
    {
        public DspParams()
        {
        }
    }
}
