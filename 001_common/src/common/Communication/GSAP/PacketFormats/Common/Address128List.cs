/*
 * Pairs a device count with a list of 16-byte addresses. The list is created on first read, so the
 * getter never returns null, and the count is never synced to it.
 */
using System.Collections.Generic;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// List of IPV6/GSAP/ISA100 Address128
    /// </summary>
    public class Address128List
    {
        private List<Address128> _listOfDevices;
        public ushort NumberOfDevices { get; set; }
        public List<Address128> ListOfDevices { get { return _listOfDevices ?? (_listOfDevices = new List<Address128>()); } set { _listOfDevices = value; } }
    }
}
