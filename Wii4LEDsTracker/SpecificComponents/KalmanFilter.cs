/*
 * A one-dimensional Kalman filter that smooths a stream of angles, with fixed noise terms q and r,
 * a running estimate x and its variance p. filter computes a new estimate but commits it only when
 * refresh is set. EstimateNoise relies on that to measure residuals without moving the state.
 */
namespace SpecificComponents
{
    public class KalmanFilter
    {
        private float x;

        private float q = 0.1f; // Prozessrauschen

        private float r = 0.1f; // Messrauschen

        private float p = 1.0f; // Schätzung der Messunsicherheit

        /// <summary>
        /// Example from the start state x=0, p=1: predictedP=1.1, kFactor≈0.917, so an input of 10
        /// gives ≈9.17 and the new p≈0.092.
        /// </summary>
        public float filter(float angle, bool refresh)
        {
            float lastFilteredAngle = this.x;
            float predictedP = p + q;
            float kFactor = predictedP / (predictedP + r);
            float filteredValue = lastFilteredAngle + kFactor * (angle - lastFilteredAngle);
            float filteredP = (1 - kFactor) * predictedP;

            if (refresh)
            {
                this.x = filteredValue;
                this.p = filteredP;
            }

            return filteredValue;

        }

        /// <summary>
        /// Needs at least two angles, because q is divided by Length-1. It only returns the
        /// estimates; the filter's own q and r are left unchanged.
        /// </summary>
        public (float q, float r) EstimateNoise(float[] angles)
        {
            // Berechnung der Frame-zu-Frame-Schwankungen für q
            float estimatedQ = 0.0f;
            for (int i = 1; i < angles.Length; i++)
            {
                float diff = angles[i] - angles[i - 1];
                estimatedQ += diff * diff;
            }
            estimatedQ /= (angles.Length - 1);

            // Berechnung der Abweichung vom gefilterten Wert für r
            float estimatedR = 0.0f;
            float liveX = this.x;
            float liveP = this.p;
            for (int i = 0; i < angles.Length; i++)
            {
                // x and p are restored after each probe, so every residual is measured against the
                // same live state.
                float error = angles[i] - this.filter(angles[i], false);
                estimatedR += error * error;
                //rset the filter
                this.x = liveX;
                this.p = liveP;
            }
            estimatedR /= (angles.Length);


            return (estimatedQ, estimatedR);
        }
    }
}
