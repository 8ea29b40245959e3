namespace GarneVel.ConfigService.ConfigService.Entity
{
    /// <summary>
    /// One offered version of a component in a staged roll-out: the share of devices (in
    /// percent, null meaning everyone) that should take it, and the filter it was offered under.
    /// </summary>
    public class AbRollOutComponent
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Filter { get; set; }

        public float? Percent { get; set; }

        /// <summary>
        /// A rollback is legal only at 100 percent.
        /// </summary>
        public bool IsRollback { get; set; }
    }
}
