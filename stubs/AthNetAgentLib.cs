// Stand-in for the COM connection-sharing agent (AthNetAgentLib): it shares one of the machine's
// adapters (the public side) to another (the private side). The machine has one sharing pair.
using System.Runtime.InteropServices;
using Atheros.Net;

namespace AthNetAgentLib
{
    public interface AthNetSharingManager
    {
        /// <summary>
        /// Gets the ids of the shared pair; both null when nothing is shared.
        /// </summary>
        void GetSharingId(ref string publicId, ref string privateId);

        /// <summary>
        /// Shares the public adapter to the private one, in place of any pair shared before.
        /// </summary>
        void Enable(string publicId, string privateId);

        void ForceDisable();
    }

    public class AthNetSharingManagerClass : AthNetSharingManager
    {
        private const int E_NOT_FOUND = unchecked((int)0x80070490);

        public void GetSharingId(ref string publicId, ref string privateId)
        {
            lock (SimulatedDevice.Sync)
            {
                publicId = SimulatedDevice.SharingPublicId;
                privateId = SimulatedDevice.SharingPrivateId;
            }
        }

        public void Enable(string publicId, string privateId)
        {
            if (SimulatedDevice.FindAdapter(publicId) == null)
            {
                throw new COMException("The public adapter is not on this machine: " + publicId, E_NOT_FOUND);
            }

            SimulatedDevice.SetSharing(publicId, privateId);
        }

        public void ForceDisable()
        {
            SimulatedDevice.SetSharing(null, null);
        }
    }
}
