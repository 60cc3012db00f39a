namespace Copy.ClimateData.ThorServiceV2
{
    /// <summary>
    /// A weather station of the climate server; Distance is in miles from the searched point.
    /// </summary>
    public class Station
    {
        public int Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Distance { get; set; }
        public double Elevation { get; set; }
        public int[] DataYears { get; set; }
    }

    /// <summary>
    /// A station's design climate data for load calculations; the arrays hold one value a month.
    /// </summary>
    public class LoadCalcWx
    {
        public double[] coolingDryBulb { get; set; }
        public double[] coolingWetBulb { get; set; }
        public double[] meanDailyRange { get; set; }
        public double elevation { get; set; }
        public double heatingDryBulb { get; set; }
        public double clearness { get; set; }
    }
}
