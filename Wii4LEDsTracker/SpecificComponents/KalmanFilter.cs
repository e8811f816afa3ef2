namespace SpecificComponents
{
    public class KalmanFilter
    {
        private float x;

        private float q = 0.1f; // Prozessrauschen

        private float r = 0.1f; // Messrauschen

        private float p = 1.0f; // Schätzung der Messunsicherheit

        public float filter(float angle, bool refresh)
        {
            float lastOfNoSmoothnessAngle = this.x;
            float predictedP_threat = p + q;
            float kFactor = predictedP_threat / (predictedP_threat + r);
            float measurement = angle;
            float filteredValue = lastOfNoSmoothnessAngle + kFactor * (measurement - lastOfNoSmoothnessAngle);
            float filteredP = (1 - kFactor) * predictedP_threat;

            if (refresh)
            {
                this.x = filteredValue;
                this.p = filteredP;
            }

            return filteredValue;

        }

        public (float q, float r) EstimateNoise(float[] angles)
        {
            // Berechnung der Frame-zu-Frame-Schwankungen für q
            float prewQ = 0.0f;
            for (int i = 1; i < angles.Length; i++)
            {
                float diff = angles[i] - angles[i - 1];
                prewQ += diff * diff;
            }
            prewQ /= (angles.Length - 1);

            // Berechnung der Abweichung vom gefilterten Wert für r
            float prewR = 0.0f;
            float liveX = this.x;
            float liveP = this.p;
            for (int i = 0; i < angles.Length; i++)
            {
                float error = angles[i] - this.filter(angles[i], false);
                prewR += error * error;
                //rset the filter
                this.x = liveX;
                this.p = liveP;
            }
            prewR /= (angles.Length);


            return (prewQ, prewR);
        }
    }
}
