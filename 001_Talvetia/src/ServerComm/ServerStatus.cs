/*
 * Three outcomes for server communication: OK, Unauthorized, or a general Error.
 */
namespace TalveTia.ServerComm
{
    public enum ServerStatus
    {
        OK,
        Unauthorized,
        Error
    }
}
