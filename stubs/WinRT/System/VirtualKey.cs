// Part of the plain stand-in of the Windows Runtime: the virtual keys of Windows.System.
namespace Windows.System
{
    public enum VirtualKey { Enter = 13 }
}
