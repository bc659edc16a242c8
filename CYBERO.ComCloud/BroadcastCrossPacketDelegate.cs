/*
 * Defines a callback type that takes one CrossPacket and returns nothing.
 */
namespace CYBERO.ComCloud;

public delegate void BroadcastCrossPacketDelegate(CrossPacket aPacket);
