/*
 * Estimates vehicle speeds from a video file or camera in a WPF window. Either start button reads
 * the distance and time settings, swaps in a new VideoCapture and starts a DispatcherTimer whose
 * period is the time setting. Each tick grabs a frame and shrinks it to 320x240. It then smooths
 * it, subtracts the background and finds blobs larger than the slider's area. It tracks the blobs
 * across frames and turns each track's centroid movement into a speed. The per-track arrays and
 * LastId carry positions from one tick to the next, so ticks must run in order on the UI thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/*include emgucv libraries*/
using Emgu.CV.Cvb;
using Emgu.CV.VideoSurveillance;
using System.Drawing;

namespace SpeedEstim
{
    using Emgu.CV;
    using Emgu.CV.CvEnum;
    using Emgu.CV.Structure;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {        
        /// <summary>
        /// GDI handle release, needed because GetHbitmap allocates a handle that .NET does not
        /// free.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        private VideoCapture _cameraCapture;
        private BackgroundSubtractor _fgDetector;
        private CvBlobDetector _blobDetector;
        private CvTracks _tracker;

        /// <summary>
        /// Drives the whole pipeline; its interval is set from the time textbox before each start.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
/// <summary>
/// Initialize variables; needed to get velocity from pixels
/// </summary>
        string videoPath;
        /// <summary>
        /// Both start at 1 and are overwritten from the textboxes on every successful start.
        /// </summary>
        int SetDistance = 1;
        int SetTime = 1;
        int[] x = new int[100];
        int[] y = new int[100];
        int[] xLast = new int[100];
        int[] yLast = new int[100];
        double[] speed = new double[100];
        double[] Distances = new double[100];
        /// <summary>
        /// Id of the last track enumerated in the previous tick; used to tell new tracks from ones
        /// already seen.
        /// </summary>
        int LastId = 0;
        int lastTemp;

        public MainWindow()
        {
            InitializeComponent();

            // MOG2 with a history of 500 frames, variance threshold 16 and shadow detection on.
            _fgDetector = new Emgu.CV.VideoSurveillance.BackgroundSubtractorMOG2(500, 16, true); /*parameters for detection*/
            _blobDetector = new CvBlobDetector();
            _tracker = new CvTracks();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                AreaLabel.Content = "Blobs with Area Less than " + (int)AreaSlider.Value + " are filtered";
                ErrorLabel.Content = "";

                // Fixing the size at 320x240 keeps pixel distances, the tracker threshold and the
                // /240 in the speed formula on one scale.
                var frame = _cameraCapture.QueryFrame().ToImage<Bgr, byte>().Resize(320, 240, Inter.Cubic).Mat;

                Mat smooth = new Mat();
                CvInvoke.GaussianBlur(frame, smooth, new System.Drawing.Size(3, 3), 1);

                Mat foregroundMask = new Mat();
                _fgDetector.Apply(smooth, foregroundMask, -1);


                CvBlobs blobs = new CvBlobs();
                _blobDetector.Detect(foregroundMask.ToImage<Gray, byte>(), blobs);
                // Blobs below the slider value are dropped before tracking, so small noise never
                // gets an Id.
                blobs.FilterByArea((int)AreaSlider.Value, int.MaxValue);

                // For 320x240 this is 280, so tracks match blobs within 2.8 pixels.
                float scale = (frame.Width + frame.Height) / 2.0f;
                _tracker.Update(blobs, 0.01 * scale, 5, 5);

                // Speed from the centroid displacement between frames:
                // distance = centroid - last centroid (in pixels of the 320x240 frame),
                // scaled by the set distance and divided by the set time
                SpeedTextbox.Clear();
                SpeedTextbox.Text = "Car ID \t Speed" + Environment.NewLine;

                foreach (var pair in _tracker)
                {
                    CvTrack b = pair.Value;
                    // The arrays hold 100 entries and are indexed by the Id modulo their length, so
                    // an Id of 100 or more takes the slot of a track long gone.
                    int i = (int)(b.Id % x.Length);
                    x[i] = (int)b.Centroid.X;
                    y[i] = (int)b.Centroid.Y;

                    // A track whose Id exceeds last tick's LastId gets its current point as its
                    // last point, so its first speed is 0 rather than a jump from a stale slot.
                    if (b.Id>LastId)
                    {
                        xLast[i] = x[i];
                        yLast[i] = y[i];
                    }

                    Distances[i] = Math.Sqrt((Math.Pow(x[i] - xLast[i], 2)) + (Math.Pow(y[i] - yLast[i], 2)));
                    // Example: 24 pixels moved, distance 1, time 40 gives 1*24/240 = 0.1, times
                    // 1000 is 100, over 40 is 2.5, times 3.6 is 9 Km/h.
                    speed[i] = 3.60 * ((1000.00*((SetDistance)*Distances[i]/240.00)) / SetTime);

                    // Stored after the speed so the next tick measures movement over one interval.
                    xLast[i] = x[i];
                    yLast[i] = y[i];

                    SpeedTextbox.Text += "Car " + b.Id + "\t" + Math.Round(speed[i],0) + " Km/h" + Environment.NewLine;

                    if (RectangleCheckBox.IsChecked == true)
                        CvInvoke.Rectangle(frame, b.BoundingBox, new MCvScalar(255.0, 255.0, 255.0), 2, LineType.EightConnected);

                    if (SpeedCheckBox.IsChecked == true)
                    { 
                        CvInvoke.PutText(frame, "ID:" + b.Id.ToString(), new System.Drawing.Point((int)Math.Round(b.Centroid.X), (int)Math.Round(b.Centroid.Y)), FontFace.HersheyPlain, 1.0, new MCvScalar(255.0, 255.0, 255.0));
                        CvInvoke.PutText(frame,"V: " + Math.Round(speed[i], 0).ToString(), new System.Drawing.Point((int)Math.Round(b.Centroid.X), (int)Math.Round(b.Centroid.Y)+15), FontFace.HersheyPlain, 1.0, new MCvScalar(122.0, 122.0, 255.0));
                    }
                    // After the loop this holds the Id of the last track enumerated, not
                    // necessarily the largest; with no tracks it keeps its old value.
                    lastTemp = (int)b.Id;
                }

                LastId = lastTemp;
                FrameImage.Source = ToBitmapSource(frame);
            }
            catch
            {
                ErrorLabel.Content = "Error :Change the camera index,Time or distance";
                timer.Stop();
                _cameraCapture.Dispose();
            }
        }

        /// <summary>
        /// A Mat passed as IImage works here. The pixels are copied into a WPF BitmapSource through
        /// a GDI bitmap handle.
        /// </summary>
        public static BitmapSource ToBitmapSource(IImage image)
        {
            using (System.Drawing.Bitmap source = image.Bitmap)
            {
                IntPtr ptr = source.GetHbitmap(); //obtain the Hbitmap

                BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    ptr,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                // Safe to delete here because CreateBitmapSourceFromHBitmap has already copied the
                // pixels.
                DeleteObject(ptr); //release the HBitmap
                return bs;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog videoFile = new OpenFileDialog();

            if (videoFile.ShowDialog(this) == true)
            {

                videoPath = videoFile.InitialDirectory + videoFile.FileName;
                // Non-numeric text, or a negative time that no interval can take, shows the error
                // label and stops playback; a zero time divides by zero in the speed formula.
                try
                {
                    SetDistance=int.Parse(distanceTextbox.Text);
                    SetTime = int.Parse(TimeTextbox.Text);
                    // The same number is both the tick period in milliseconds and the divisor in
                    // the speed formula.
                    timer.Interval = TimeSpan.FromMilliseconds(SetTime);
                }
                catch
                {
                    ErrorLabel.Content = "Error :Change the camera index,Time or distance";
                    timer.Stop();
                    return;
                }

                timer.Stop();

                try
                {
                    // On the first start there is no capture yet; the empty catch absorbs that.
                    _cameraCapture.Dispose();

                }
                catch
                { }

                // Removing before adding keeps exactly one handler attached however many times a
                // start button is clicked.
                timer.Tick -= new EventHandler(timer_Tick);
                timer.Tick += new EventHandler(timer_Tick);

                _cameraCapture = new VideoCapture(videoPath);
                timer.Start();
            }

        }

        /// <summary>
        /// Same flow as the file button, but it also parses a camera index and opens that device
        /// instead of a file path.
        /// </summary>
        private void StartCameraBTN_Click(object sender, RoutedEventArgs e)
        {
            int camIndex;
            try
            {
                SetDistance=int.Parse(distanceTextbox.Text);
                SetTime = int.Parse(TimeTextbox.Text);
                camIndex = Int32.Parse(CamIndexTextbox.Text);
                timer.Interval = TimeSpan.FromMilliseconds(SetTime);
            }
            catch
            {
                ErrorLabel.Content = "Error :Change the camera index,Time or distance";
                timer.Stop();
                return;
            }

            timer.Stop();

            try
            {
                _cameraCapture.Dispose();
                
            }
            catch
            { }

            
            timer.Tick -= new EventHandler(timer_Tick);
            timer.Tick += new EventHandler(timer_Tick);

            _cameraCapture = new VideoCapture(camIndex);
            timer.Start();
        }

    }
}
