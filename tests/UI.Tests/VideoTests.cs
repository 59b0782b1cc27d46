using System.Windows.Forms;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// The video window through ClrUI, against the laser radar stand-in and the camera library
    /// stand-in (stubs/video).
    /// </summary>
    public class VideoTests : IClassFixture<Fixture>
    {
        readonly Fixture _fx;

        public VideoTests(Fixture fx)
        {
            _fx = fx;
            _fx.Connect();
        }

        [Fact]
        public void ShowVideoWindowFetchesConfigurationPositionFocusAndZoom()
        {
            _fx.Controller.MoveTo(0.3, 0.1);
            _fx.WaitReady();
            _fx.Controller.SetCameraZoom(2.5);
            _fx.WaitReady();
            _fx.Controller.SetCameraFocus(3.0);
            _fx.WaitReady();

            Form host = null;
            Ui.Run(() =>
            {
                host = new Form();
                host.Show();
                _fx.UI.ShowVideoWindow(host.Handle, false, false);
            });
            object video = Ui.Get<object>(_fx.UI, "_video");
            try
            {
                // A step that finds the session busy (the first one can meet ShowVideoWindow's own
                // position request) goes out again on the 7 s retry.
                Wait.Until(() => Ui.Get<int>(video, "_currentTask") == 6, 60000);
                Assert.Equal(1, Ui.Get<int>(video, "_cameraModel"));
                Assert.False(Ui.Get<bool>(video, "_cpmEnabled"));
                Assert.Equal(0.3, Ui.Get<double>(video, "_currentAz"), 9);
                Assert.Equal(0.1, Ui.Get<double>(video, "_currentEl"), 9);
                Assert.Equal(3.0, Ui.Get<double>(video, "_cameraFocus"));
                Assert.Equal(2.5, Ui.Get<double>(video, "_cameraZoom"));
                Assert.Equal("Retrieved Camera Focus: OK", Ui.Get<string>(video, "_status"));
            }
            finally
            {
                Ui.Run(() =>
                {
                    _fx.UI.StopVideo();
                    host.Close();
                });
            }
        }
    }
}
