/*
 * Wraps a native video library that shows a camera stream and converts between image pixels and
 * positioner angles, and drives a startup sequence that feeds it the device's settings. After
 * InitializeVideo attaches controller event handlers and StartVideoSteam opens the stream, a
 * background thread issues the first request. Each matching reply advances _currentTask through
 * camera configuration, calibration configuration, position, focus and zoom until it reaches the
 * initialized state. A 7-second timer reissues the pending request when no reply arrives. Replies
 * that don't match the awaited transaction still update position, focus or zoom and refresh
 * rotation and the crosshair.
 */
using System;
using System.Runtime.InteropServices;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using System.Threading;
using System.Diagnostics;

namespace Ralronix.CLR.UI.ClrCtrls
{
    internal class VideoAccess
    {
        public VideoAccess()
        {
        }

        #region Video.DLL

        /// <summary>
        /// Each import binds to the export of the same name in video.dll. Most public wrappers
        /// below forward their arguments to these unchanged.
        /// </summary>
        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void PauseVideo();
        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern int StartVideo(IntPtr handle, bool flipHorizontal, bool invertedScanner);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void CloseVideo();

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void SetRotation(double rotation);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void SetVideoMode(bool silentVideo, int DirectX);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void ClearLines();

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void AddLine(Int64 x1, Int64 y1, Int64 x2, Int64 y2);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void SetRotationOffset(double offSet);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetVideoFrame(bool rotated);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void ShowVideoConfigDlg();

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        /*Compute the proper positioner commands (delta angles) that will bring an image feature at point x-y (in pixels coordinate system) into
        alignment with crosshairs. u-v system assumes coordinate origin at the center of the array and up to the right (flipped y axis)*/
        public static extern int ImagePtsToAzElDelta(double imageAz, double imageEl, double zoom, double focus, double goalPixelX, double goalPixelY, ref double deltaAz, ref double deltaEl, bool fromCapture);
        
        [DllImport("video.dll", CharSet = CharSet.Auto)]
        /*Obtain x-y image pixel coordinates where an object would appear on the array, given positioner az-el and zoom*/
        public static extern int AzElDeltaToImagePts(ref double dX, ref double dY, double az, double el, double azDelta, double elDelta, double zoom, double range, bool fromCapture);
 
        [DllImport("video.dll", CharSet = CharSet.Auto)]
        //Finds the center of the crosshair so that it can be referenced in triangulation routines
        public static extern int FindCrosshairCenter(double range, double az, double el);
        [DllImport("video.dll", CharSet = CharSet.Auto)]
        //used to evaluate Circle Pointing Model, CPM
        public static extern void SetCameraState(double zoom, double focus);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        /*sets the x-y location of the 7 crosshairs used when finding crosshair center*/
        public static extern int SetCrosshair(int id);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void MoveTo(Int64 x, Int64 y);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void LineTo(Int64 x, Int64 y);

        [DllImport("video.dll", CharSet = CharSet.Auto)]
        public static extern void SetCrosshairColor(float r, float g, float b);
        #endregion

        /// <summary>
        /// These are the steps of the startup sequence in run order. OnTaskComplete advances by
        /// incrementing, so the values must stay consecutive, with _initialized last and
        /// _uninitializedState below the first step.
        /// </summary>
        private const int _uninitializedState = 0;
        private const int _getCameraConfig = 1;
        private const int _getCameraCal = 2;
        private const int _getPosition = 3;
        private const int _getFocus = 4;
        private const int _getZoom = 5;
        private const int _initialized = 6;

        /// <summary>
        /// Transaction ID of the request now awaited, which tells a step's reply apart from
        /// unsolicited updates. Each reissued request overwrites it, so a late answer to an earlier
        /// attempt counts as unsolicited.
        /// </summary>
        private int _nIDWaiting = -1;
        /// <summary>
        /// Stays -1 until a focus reply arrives. Zoom replies pass it to SetCameraState, which is
        /// why the focus step runs before the zoom step.
        /// </summary>
        private double _cameraFocus = -1;
        private double _cameraZoom = -1;

        /// <summary>
        /// OnTaskComplete is attached to this event in InitializeVideo, while the reply handlers
        /// call OnTaskComplete directly.
        /// </summary>
        private delegate void TaskCompleteHandler(object source, TaskCompleteArgs e);
        private event TaskCompleteHandler TaskComplete;

        private ClrController _controller = null;
        public ClrController Controller
        {
            get
            {
                return _controller;
            }
            set
            {
                _controller = value;
            }
        }

        private CfgGeneric _cfgGeneric = null;
        private bool _cpmEnabled = false;
        /// <summary>
        /// Stays -1 until the sensor calibration configuration is parsed.
        /// </summary>
        private int _cameraModel = -1;
        
        /// <summary>
        /// Kept in radians as received and converted to degrees only when passed to the native
        /// library.
        /// </summary>
        private double _currentAz = 0;
        private double _currentEl = 0;
        private double _currentRange = 0;

        /// <summary>
        /// The step that PerformTasks issues. It is read and changed by the worker thread, timer
        /// callbacks and controller event handlers.
        /// </summary>
        private int _currentTask;

        #region Public Functions
        /// <summary>
        /// Returns false and changes nothing when controller is null. Otherwise the handlers are
        /// attached, and a new timer that is not yet started replaces any old one; it runs only
        /// once PerformTasks starts it.
        /// </summary>
        public bool InitializeVideo(ClrController controller)
        {
            bool success = false;
            _controller = controller;
            if(_controller != null)
            {
                success = true;
                _controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<Comm.TxnClrConfiguration>>(OnConfiguration);
                _controller.OnPosition += new EventHandler<ClrEventArgsTxn<Comm.TxnClrPosition>>(OnPosition);
                _controller.OnCameraFocus += new EventHandler<ClrEventArgsTxn<Comm.TxnClrCameraFocus>>(OnCameraFocus);
                _controller.OnCameraZoom += new EventHandler<ClrEventArgsTxn<Comm.TxnClrCameraZoom>>(OnCameraZoom);
                TaskComplete += new TaskCompleteHandler(OnTaskComplete);

                KillTimer();
                CreateTimer();
            }
            return success;
        }

        /// <summary>
        /// Returns Comm_NotConnected without a controller, Connecting when StartVideo returns zero
        /// or less, and Success otherwise. The 180-degree offset is set before the startup sequence
        /// begins, so a camera model of 1 found during it can replace that offset with 0.
        /// </summary>
        public int StartVideoSteam(IntPtr videoWindowHandle, bool flipHorizontal, bool invertedScanner)
        {
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            int success = StartVideo(videoWindowHandle, flipHorizontal, invertedScanner);
            if (success > 0)
            {
                SetRotationOffset(180.0);
                InitializeVideoConfigurations();
            }
            else
            {
                return (int)Comm.ClrErrors.Connecting;
            }
            return (int)Comm.ClrErrors.Success;
        }

        /// <summary>
        /// Closes the stream, detaches the handlers attached in InitializeVideo and disposes the
        /// timer. Removing a newly built delegate works because delegate equality compares target
        /// and method.
        /// </summary>
        public void StopVideoStream()
        {
            CloseVideo();
            _controller.OnConfiguration -= new EventHandler<ClrEventArgsTxn<Comm.TxnClrConfiguration>>(OnConfiguration);
            _controller.OnPosition -= new EventHandler<ClrEventArgsTxn<Comm.TxnClrPosition>>(OnPosition);
            _controller.OnCameraFocus -= new EventHandler<ClrEventArgsTxn<Comm.TxnClrCameraFocus>>(OnCameraFocus);
            _controller.OnCameraZoom -= new EventHandler<ClrEventArgsTxn<Comm.TxnClrCameraZoom>>(OnCameraZoom);
            TaskComplete -= new TaskCompleteHandler(OnTaskComplete);
            KillTimer();
        }

        /// <summary>
        /// Takes radians and passes degrees, so an azimuth of π/2 gives SetRotation(90).
        /// </summary>
        public void SetVideoRotation(double currentAzimuth)
        {
            double az = RadiansToDegrees(currentAzimuth);
            SetRotation(az);
        }

        /// <summary>
        /// This wrapper and the ones down to SetVideoCrosshairColor call the native functions
        /// directly, with no checks, unit conversion or state changes.
        /// </summary>
        public void SetVideoStreamMode(bool silentVideo, int directX)
        {
            SetVideoMode(silentVideo, directX);
        }

        public void ClearVideoLines()
        {
            ClearLines();
        }

        public void AddVideoLine(long x1, long y1, long x2, long y2)
        {
            AddLine(x1, y1, x2, y2);
        }

        public void SetVideoRotationOffset(double offset)
        {
            SetRotationOffset(offset);
        }
        
        public IntPtr GetFrameFromVideo(bool rotated)
        {
            return GetVideoFrame(rotated);
        }

        public void DisplayVideoConfigDialog()
        {
            ShowVideoConfigDlg();
        }

        /// <summary>
        /// The native call writes deltaAz and deltaEl, and its int result comes back unchanged for
        /// the caller to interpret.
        /// </summary>
        public int VideoImagePtsToAzElDelta(double imageAz, double imageEl, double zoom, double focus, double goalPixelX, double goalPixelY, ref double deltaAz, ref double deltaEl, bool fromCapture)
        {
            return ImagePtsToAzElDelta(imageAz, imageEl, zoom, focus, goalPixelX, goalPixelY, ref deltaAz, ref deltaEl, fromCapture);
        }

        public int VideoAzElDeltaToImagePts(ref double dX, ref double dY, double az, double el, double azDelta, double elDelta, double zoom, double range, bool fromCapture)
        {
            return AzElDeltaToImagePts(ref dX, ref dY, az, el, azDelta, elDelta, zoom, range, fromCapture);
        }

        public int FindVideoCrosshairCenter(double range, double az, double el)
        {
            return FindCrosshairCenter(range,az,el);
        }

        public void SetVideoCameraState(double zoom, double focus)
        {
            SetCameraState(zoom,focus);
        }

        public int SetVideoCrosshair(int id)
        {
            return SetCrosshair(id);
        }

        public void MoveToVideoPoint(long x, long y)
        {
            MoveTo(x,y);
        }

        public void LineToVideoPoint(long x, long y)
        {
            LineTo(x,y);
        }

        public void SetVideoCrosshairColor(float r, float g, float b)
        {
            SetCrosshairColor(r,g,b);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Retrieves the camera calibration (circle pointing model) configuration from the controller
        /// </summary>
        /// <returns></returns>
        private int GetCameraCalConfig()
        {
            // Requests the CPM group and stores the returned ID in _nIDWaiting so OnConfiguration
            // can recognise the reply. With no controller, nothing is sent and _nIDWaiting keeps
            // its old value.
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            _nIDWaiting = _controller.GetConfig(ConfigType.CfgGroup_CPM, true);
            return _nIDWaiting;
        }

        /// <summary>
        /// Retrieves the sensor configuration parameters from the controller
        /// </summary>
        /// <returns></returns>
        private int GetCameraConfig()
        {
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            // Requests the SensorCal group with the same ID bookkeeping. If no reply comes, the
            // already running timer repeats this request.
            _nIDWaiting = _controller.GetConfig(ConfigType.CfgGroup_SensorCal, true);
            return _nIDWaiting;
        }

        /// <summary>
        /// Handle rcvd Configuration from Laser Radar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConfiguration(object sender, ClrEventArgsTxn<Comm.TxnClrConfiguration> e)
        {
            // Only a successful reply to the awaited request counts. Any other configuration event
            // is ignored here, which leaves the step for the timer to reissue.
            if (e.TransID == _nIDWaiting && e.Success == true)
            {
                _cfgGeneric = e.Txn.ConfigData as CfgGeneric;
                // The group type in the reply, not _currentTask, decides which branch runs, so
                // each reply completes one step.
                if (_cfgGeneric.ConfigType == ConfigType.CfgGroup_SensorCal)
                {
                    // The key is looked up with a null section. If the value doesn't parse as an
                    // integer, the step stays pending and the timeout repeats the request.
                    string strCamModel = _cfgGeneric[null, "CameraModel"];
                    int camModel = 0;
                    bool success = int.TryParse(strCamModel, out camModel);
                    if (success)
                    {
                        _cameraModel = camModel;
                        // Model 1 replaces the 180-degree offset set by StartVideoSteam.
                        if (_cameraModel == 1)
                        {
                            SetRotationOffset(0.0);
                        }
                        _status = "Retrieved Camera Configuration: OK";
                        _taskArgs = new TaskCompleteArgs(_currentTask);
                        OnTaskComplete(this, _taskArgs);
                    }
                }
                if (_cfgGeneric.ConfigType == ConfigType.CfgGroup_CPM)
                {
                    // Enable must parse as true or false, in any case. Any other text leaves the
                    // step pending for the timer.
                    string strCPMEnabled = _cfgGeneric["CirclePointingModel", "Enable"];
                    bool cpmEnabled = false;
                    bool success = bool.TryParse(strCPMEnabled, out cpmEnabled);
                    if (success)
                    {
                        _cpmEnabled = cpmEnabled;
                        _status = "Retrieved Camera Calibration Configuration: OK";
                        _taskArgs = new TaskCompleteArgs(_currentTask);
                        OnTaskComplete(this, _taskArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the current azimuth and elevation from the controller
        /// </summary>
        /// <returns></returns>
        private int GetCurrentPosition()
        {
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            _nIDWaiting = _controller.GetPosition();
            return _nIDWaiting;
        }

        /// <summary>
        /// Handle rcvd Position from Laser Radar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPosition(object sender, ClrEventArgsTxn<Comm.TxnClrPosition> e)
        {
            // A matching reply completes the position step even when it failed, in which case the
            // earlier az, el and range stay. The _initialized check keeps a late matching reply
            // from moving past the last step.
            if (e.TransID == _nIDWaiting)
            {
                if (e.Success)
                {
                    _currentAz = e.Txn.Az;
                    _currentEl = e.Txn.El;
                    _currentRange = e.Txn.Range;
                }
                if (_currentTask != _initialized)
                {
                    _status = "Retrieved Current Position: OK";
                    SetRotation(RadiansToDegrees(_currentAz));
                    _taskArgs = new TaskCompleteArgs(_currentTask);
                    OnTaskComplete(this, _taskArgs);
                }
            }
            else
            {
                // Unsolicited position events store the new position, rotate the video to the
                // azimuth and recompute the crosshair center from range and the angles in degrees.
                if (e.Success)
                {
                    _currentAz = e.Txn.Az;
                    _currentEl = e.Txn.El;
                    _currentRange = e.Txn.Range;
                    double az = RadiansToDegrees(_currentAz);
                    SetRotation(az);
                    double el = RadiansToDegrees(_currentEl);
                    System.Diagnostics.Trace.WriteLine(string.Format("Current az: {0}", _currentAz));
                    FindCrosshairCenter(_currentRange, az, el);
                }
            }
        }
        
        /// <summary>
        /// Retrieves the current focus from the controller
        /// </summary>
        /// <returns></returns>
        private int GetCameraFocus()
        {
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            _nIDWaiting = _controller.GetCameraFocus();
            return _nIDWaiting;
        }

        /// <summary>
        /// Handle rcvd Camera Focus from Laser Radar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCameraFocus(object sender, ClrEventArgsTxn<Comm.TxnClrCameraFocus> e)
        {
            // As in OnPosition, a matching reply completes the step even on failure, and
            // _cameraFocus keeps its earlier value (-1 if never set). Unmatched events only record
            // a successful focus; the native camera state picks it up at the next zoom reply.
            if (e.TransID == _nIDWaiting)
            {
                if (e.Success)
                {
                    _cameraFocus = e.Txn.CameraFocus;
                }
                if (_currentTask != _initialized)
                {
                    _status = "Retrieved Camera Focus: OK";
                    _taskArgs = new TaskCompleteArgs(_currentTask);
                    OnTaskComplete(this, _taskArgs);
                }
            }
            else
            {
                if (e.Success)
                {
                    _cameraFocus = e.Txn.CameraFocus;
                }
            }
        }

        /// <summary>
        /// Retrieves the current zoom from the controller
        /// </summary>
        /// <returns></returns>
        private int GetCameraZoom()
        {
            if (_controller == null) return (int)Comm.ClrErrors.Comm_NotConnected;
            _nIDWaiting = _controller.GetCameraZoom();
            return _nIDWaiting;
        }

        /// <summary>
        /// Handle rcvd Camera Zoom from Laser Radar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCameraZoom(object sender, ClrEventArgsTxn<Comm.TxnClrCameraZoom> e)
        {
            // Unlike the other steps, the zoom step completes only on success, and a failed reply
            // is left for the timer to reissue. On success, the native camera state gets the new
            // zoom with the stored focus, and the crosshair center is recomputed from the stored
            // position.
            if (e.TransID == _nIDWaiting)
            {
                if (e.Success)
                {
                    _cameraZoom = e.Txn.CameraZoom;
                    SetCameraState(_cameraZoom, _cameraFocus);
                    double az = RadiansToDegrees(_currentAz);
                    double el = RadiansToDegrees(_currentEl);
                    FindCrosshairCenter(_currentRange, az, el);
                    _taskArgs = new TaskCompleteArgs(_currentTask);
                    OnTaskComplete(this, _taskArgs);
                }
            }
            else
            {
                if (e.Success)
                {
                    _cameraZoom = e.Txn.CameraZoom;
                    SetCameraState(_cameraZoom, _cameraFocus);
                    double az = RadiansToDegrees(_currentAz);
                    double el = RadiansToDegrees(_currentEl);
                    FindCrosshairCenter(_currentRange, az, el);
                }
            }
        }

        private double RadiansToDegrees(double radians)
        {
            // Multiplies by 180/π, so π radians gives 180 degrees.
            return radians * (180 / Math.PI);
        }

        private int InitializeVideoConfigurations()
        {
            // Ends at _getCameraConfig, the first real step. The timer is recreated if
            // StopVideoStream or a finished sequence disposed it.
            _currentTask = _uninitializedState;
            _currentTask = _getCameraConfig;
            if (_timer == null)
                CreateTimer();
            // The first request runs on a background thread so the caller returns at once. Later
            // steps run on whichever thread delivers the reply or the timeout.
            _threadInitializationTasks = new Thread(PerformTasks);
            _threadInitializationTasks.IsBackground = true;
            _threadInitializationTasks.Start();
            return (int)Comm.ClrErrors.Success;
        }
        private Thread _threadInitializationTasks;

        private void CreateTimer()
        {
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTaskTimeout);
            // Fires every 7000 ms while started and, with AutoReset at its default, repeats until
            // stopped. Elapsed runs on a thread-pool thread because no synchronizing object is
            // set.
            _timer.Interval = 7000;
        }

        private System.Timers.Timer _timer;
        private int _retryCount;
        private string _status;

        /// <summary>
        /// Handles the sequence of gathering important configuration parameters to video driver
        /// </summary>
        private void PerformTasks()
        {
            // Stopping and then starting restarts the 7-second wait, so each issued request gets
            // the full timeout.
            if (_timer.Enabled) _timer.Stop();
            _timer.Start();
            switch (_currentTask)
            {
                case _getCameraConfig:
                    {
                        GetCameraConfig();
                        break;
                    }
                case _getCameraCal:
                    {
                        GetCameraCalConfig();
                        break;
                    }
                case _getPosition:
                    {
                        GetCurrentPosition();
                        break;
                    }
                case _getFocus:
                    {
                        GetCameraFocus();
                        break;
                    }
                case _getZoom:
                    {
                        GetCameraZoom();
                        break;
                    }
                case _initialized:
                    {
                        // The sequence is finished, so the timer started above is stopped and
                        // disposed and no more retries happen.
                        KillTimer();
                        break;
                    }
                default:
                    // Any value outside the known steps also ends the retries.
                    if (_timer.Enabled) KillTimer();
                    break;
            }
        }

        private void KillTimer()
        {
            // Does nothing when there is no timer. Afterward _timer is null until CreateTimer runs
            // again.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Close();
                _timer = null;
            }
        }

        private TaskCompleteArgs _taskArgs = null;

        /// <summary>
        /// Resets the timer, increments the current task and performs the next task
        /// </summary>
        private void OnTaskComplete(object source, TaskCompleteArgs e)
        {
            // Stopping first keeps a timeout from repeating the finished step, and PerformTasks
            // restarts the timer for the next one. For example, after a successful zoom reply
            // _currentTask goes from 5 to 6, and PerformTasks then disposes the timer.
            _timer.Stop();
            _currentTask++;
            PerformTasks();
        }

        /// <summary>
        /// Repeats the last issued task
        /// </summary>
        private void OnTaskTimeout(object source, System.Timers.ElapsedEventArgs e)
        {
            // Waits 300 ms, then reissues the request for the unchanged _currentTask; the new
            // transaction ID replaces _nIDWaiting.
            Thread.Sleep(300);
            PerformTasks();
        }

        #endregion
    }
}

/// <summary>
/// Holds the step number that was current when a step completed.
/// </summary>
public class TaskCompleteArgs : EventArgs
{
    public int CurrentTask;

    public TaskCompleteArgs(int currentTask)
    {
        CurrentTask = currentTask;
    }
}
