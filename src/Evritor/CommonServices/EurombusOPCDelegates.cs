/*
 * Managed log callback that receives one plain message string.
 */
namespace Evritor.CommonServices
{
    public delegate void EurombusOPCOnLogUpdateEventHandler(string logMessage);
}
