// Controller input sent over the network (only held in NetMain's lists)
public class ControllerPacket
{
}
