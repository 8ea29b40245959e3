namespace GarneVel.ConfigService.ConfigService.Entity
{
    /// <summary>
    /// The remembered draw for one offered version: the percent it was last drawn at and whether
    /// this device was picked.
    /// </summary>
    public class UpdateCandidate
    {
        public string Version { get; set; }

        public string Filter { get; set; }

        public float? Percent { get; set; }

        public bool Picked { get; set; }
    }
}
