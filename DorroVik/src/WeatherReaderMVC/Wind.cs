/*
 * Holds one wind reading: a nullable speed, which is null when no value is set, and a direction
 * from WindDirections.
 */
namespace WeatherReaderMVC
{
    /// <summary>
    /// Contains wind information.
    /// </summary>
    public class Wind
    {
        private double? speed;
        private WindDirections direction;
        
        public double? Speed 
        {
            get { return speed; }
            set { speed = value; }
        }
        public WindDirections Direction 
        {
            get { return direction; }
            set { direction = value; }
        }
    }
}
