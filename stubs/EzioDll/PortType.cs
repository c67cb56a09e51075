// Stands in for the Godex EZio SDK (EzioDll): the port kinds a printer is opened on.
namespace EzioDll
{
    public enum PortType
    {
        USB
    }
}
