/*
 * Derives network and broadcast addresses from an address and subnet mask, byte by byte, and
 * compares two addresses by their network part. Both helpers throw ArgumentException when the
 * address and mask differ in length, for example an IPv4 address with an IPv6 mask.
 */
using System;
using System.Net;

public static class IPAddressExtensions {
	public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask) {
        byte[] ipAddressBytes = address.GetAddressBytes();
        byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

        if (ipAddressBytes.Length != subnetMaskBytes.Length) {
            throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
        }

        byte[] broadcastAddress = new byte[ipAddressBytes.Length];
        for (int i = 0; i < broadcastAddress.Length; i++) {
          // XOR with 255 flips the mask byte, so every host bit becomes one; e.g. address byte 10
          // with mask byte 240 gives 10 | 15 = 15, and with mask byte 0 gives 255.
          broadcastAddress[i] = (byte)(ipAddressBytes[i] | (subnetMaskBytes[i] ^ 255));
        }
        return new IPAddress(broadcastAddress);
	}

	public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask) {
        byte[] ipAddressBytes = address.GetAddressBytes();
        byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

        if (ipAddressBytes.Length != subnetMaskBytes.Length) {
            throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
        }

        byte[] networkAddress = new byte[ipAddressBytes.Length];
        for (int i = 0; i < networkAddress.Length; i++) {
          // Keeps only the bits the mask keeps; e.g. address byte 10 with mask byte 240 gives 0,
          // and with mask byte 255 gives 10.
          networkAddress[i] = (byte)(ipAddressBytes[i] & (subnetMaskBytes[i]));
        }
        return new IPAddress(networkAddress);
    }

    /// <summary>
    /// The receiver is the address being tested; the same mask is applied to both addresses, so a
    /// length mismatch throws from GetNetworkAddress.
    /// </summary>
    public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask) {
        IPAddress network1 = address.GetNetworkAddress(subnetMask);
        IPAddress network2 = address2.GetNetworkAddress(subnetMask);

        return network1.Equals(network2);
    }
}
