// Stand-in for Emgu CV's Cvb: blobs labelled by OpenCvSharp's connected components, and a tracker of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV.Cvb
{
    internal class CvBlob
    {
        internal int Area;
        internal PointF Centroid;
        internal System.Drawing.Rectangle BoundingBox;
    }

    public class CvBlobs
    {
        internal readonly List<CvBlob> Blobs = new List<CvBlob>();

        /// <summary>
        /// Keeps the blobs whose area lies in [minArea, maxArea].
        /// </summary>
        public void FilterByArea(int minArea, int maxArea)
        {
            Blobs.RemoveAll(blob => blob.Area < minArea || blob.Area > maxArea);
        }
    }

    public class CvBlobDetector
    {
        /// <summary>
        /// Replaces the blobs with the connected non-zero regions of the image.
        /// </summary>
        public void Detect(Image<Gray, byte> img, CvBlobs blobs)
        {
            blobs.Blobs.Clear();
            using (var labels = new OpenCvSharp.Mat())
            using (var stats = new OpenCvSharp.Mat())
            using (var centroids = new OpenCvSharp.Mat())
            {
                int count = Cv2.ConnectedComponentsWithStats(img.Cv, labels, stats, centroids);
                // Label 0 is the background.
                for (int label = 1; label < count; label++)
                {
                    blobs.Blobs.Add(new CvBlob
                    {
                        Area = stats.At<int>(label, (int)ConnectedComponentsTypes.Area),
                        Centroid = new PointF((float)centroids.At<double>(label, 0), (float)centroids.At<double>(label, 1)),
                        BoundingBox = new System.Drawing.Rectangle(
                            stats.At<int>(label, (int)ConnectedComponentsTypes.Left),
                            stats.At<int>(label, (int)ConnectedComponentsTypes.Top),
                            stats.At<int>(label, (int)ConnectedComponentsTypes.Width),
                            stats.At<int>(label, (int)ConnectedComponentsTypes.Height))
                    });
                }
            }
        }
    }

    public class CvTrack
    {
        internal int Matched;
        internal int Unmatched;

        public uint Id { get; internal set; }

        public PointF Centroid { get; internal set; }

        public System.Drawing.Rectangle BoundingBox { get; internal set; }
    }

    /// <summary>
    /// The tracks, enumerated as pairs of Id and track in rising Id order.
    /// </summary>
    public class CvTracks : IEnumerable<KeyValuePair<uint, CvTrack>>
    {
        private readonly SortedDictionary<uint, CvTrack> _tracks = new SortedDictionary<uint, CvTrack>();
        private uint _lastId;

        /// <summary>
        /// Each blob continues the nearest track not yet taken in this frame whose bounding box lies within
        /// thDistance of the blob's centroid, or starts a new track with the next Id. A track that no blob
        /// continued is dropped once unmatched for more than thInactive frames in a row, or at once if it
        /// had been matched fewer than thActive times.
        /// </summary>
        public void Update(CvBlobs blobs, double thDistance, int thInactive, int thActive)
        {
            var taken = new HashSet<CvTrack>();
            foreach (CvBlob blob in blobs.Blobs)
            {
                CvTrack nearest = null;
                double nearestDistance = thDistance;
                foreach (CvTrack track in _tracks.Values.Where(track => !taken.Contains(track)))
                {
                    double distance = Distance(blob.Centroid, track.BoundingBox);
                    if (distance <= nearestDistance && (nearest == null || distance < nearestDistance))
                    {
                        nearest = track;
                        nearestDistance = distance;
                    }
                }

                if (nearest == null)
                {
                    nearest = new CvTrack { Id = ++_lastId };
                    _tracks.Add(nearest.Id, nearest);
                }
                nearest.Centroid = blob.Centroid;
                nearest.BoundingBox = blob.BoundingBox;
                nearest.Matched++;
                nearest.Unmatched = 0;
                taken.Add(nearest);
            }

            foreach (CvTrack track in _tracks.Values.Where(track => !taken.Contains(track)).ToList())
            {
                track.Unmatched++;
                if (track.Unmatched > thInactive || track.Matched < thActive)
                    _tracks.Remove(track.Id);
            }
        }

        /// <summary>
        /// The distance from a point to a box of pixels, 0 where the point lies inside it.
        /// </summary>
        private static double Distance(PointF point, System.Drawing.Rectangle box)
        {
            double dx = Math.Max(Math.Max(box.Left - point.X, point.X - (box.Right - 1)), 0);
            double dy = Math.Max(Math.Max(box.Top - point.Y, point.Y - (box.Bottom - 1)), 0);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public IEnumerator<KeyValuePair<uint, CvTrack>> GetEnumerator()
        {
            return _tracks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
