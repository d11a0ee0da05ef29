namespace SafeCP.Core
{
    internal class PhysicalDisk
    {
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public long Length { get; set; }

        /// <summary>
        /// The device path, for example \\.\PHYSICALDRIVE0.
        /// </summary>
        public string Path { get; set; }

        public string LengthString => Length.GetByteSizeText(false);
    }
}
