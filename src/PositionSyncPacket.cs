// One car's state as sent over the network, applied by Car.NetSetPosition
public class PositionSyncPacket
{
    public bool crashed;
    public float carPosition;
    public float carSpeed;
    public uint timeStamp;
    public float controlMag;
    public int Gear;
    public bool brakingHard, isStopped, hasSpun, crossedFinish, collision;
    public int indexOfCollisionCar;
}
