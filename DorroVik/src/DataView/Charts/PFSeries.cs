/*
 * A line series that finds non-interpolated tracker hits with its own nearest-point search and
 * wraps them in a PFTracker, so the tooltip's Y value is relabeled by PFAxis. Interpolated hits
 * come from the OxyPlot base search unchanged.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace DorroVik.DataView.Charts
{
    public class PFSeries : OxyPlot.Series.LineSeries
    {
        public PFSeries(string title)
        {
            Title = title;
        }

        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            // If interpolation is requested but the series does not allow it, no hit is reported.
            if (interpolate && !CanTrackerInterpolatePoints)
            {
                return null;
            }
            else
            {
                if (!interpolate)
                {
                    return GetNearestPointInternal(this.Points, point);
                }
                else
                {
                    return base.GetNearestInterpolatedPointInternal(this.Points, point);
                }
            }
        }

        private new TrackerHitResult GetNearestPointInternal(IEnumerable<DataPoint> points, ScreenPoint point)
        {
            ScreenPoint nearestPt = new ScreenPoint();
            DataPoint item = DataPoint.Undefined;
            double targetIndex = -1;
            double minimumDistance = double.MaxValue;
            int targetIndexInt = 0;

            // Linear scan by squared screen distance. The first point with the strictly smallest
            // distance wins, so ties keep the earlier point.
            foreach (var dp in points)
            {
                if (!IsValidPoint(dp))
                {
                    continue;
                }

                var screenPoint = Transform(dp);
                var d2 = (screenPoint - point).LengthSquared;
                if (d2 < minimumDistance)
                {
                    item = dp;
                    nearestPt = screenPoint;
                    minimumDistance = d2;
                    targetIndex = targetIndexInt;
                }

                // The counter advances only for valid points, so skipped points are not counted in
                // the index passed to GetItem and stored in Index.
                targetIndexInt++;
            }

            if (minimumDistance < double.MaxValue)
            {
                return new PFTracker(this, item, nearestPt, this.GetItem((int)targetIndex)) { Index = targetIndex };
            }

            // Reached when there are no points or only invalid ones, because the minimum never
            // drops below MaxValue.
            return null;
        }
    }
}
