// Stand-in for the Bing Maps Silverlight Control's Location (the map control is not rebuilt):
// the members that Plots uses.
namespace Microsoft.Maps.MapControl
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
