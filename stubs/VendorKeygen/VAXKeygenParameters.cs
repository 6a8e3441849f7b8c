// Stand-in for the vendor's licence-key parameters (VAXKeygenParameters, which VendorFeatures and
// EmbeddedVendorFeatures of 028 src/VendorSpecific/DIExtensions.cs name), which the first commit does not
// hold. It maps nothing: CharacterMap and OrderMap are empty, and GetRandomOrderKey and GetIdentifierType
// throw, so no licence key can be made or read with it and licensing stays in force (the program runs in
// the trial a fresh install starts).
using System;
using ProtectorNet.CommonActors;

namespace VendorSpecific
{
    public class VAXKeygenParameters : IKeygenParameters
    {
        public byte GetRandomOrderKey(ServerIdentity identity) => throw new InvalidOperationException("Invalid Key");

        public ServerIdentityType GetIdentifierType(string orderKey) => throw new InvalidOperationException("Invalid Key");

        public char[] CharacterMap { get; private set; } = new char[0];

        public int[][] OrderMap { get; private set; } = new int[0][];
    }
}
