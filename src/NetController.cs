// A remote player's controller (only held in NetMain's list)
public class NetController
{
}
