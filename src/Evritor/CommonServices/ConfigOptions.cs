/*
 * Three configuration choices: restore, use defaults, or upload new.
 */
namespace Evritor.CommonServices
{
    public enum ConfigOptions
    {
        RestoreConfig,
        DefaultConfig,
        UploadNewConfig
    }
}
