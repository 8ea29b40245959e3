namespace Common.Model.Device
{
    /// <summary>
    /// What the uploads say about the machine: its BIOS identity, its system and its device id.
    /// </summary>
    public class MachineInfo
    {
        public Biosinfo BiosInfo { get; set; }

        public OSInfo OSInfo { get; set; }

        public string DeviceId { get; set; }
    }
}
