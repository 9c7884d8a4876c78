/*
 * Holds no members; FindAssem passes typeof(Lib) so that embedded library resources are looked up
 * under this namespace.
 */
namespace Infra.Net.BCHttps.lib
{
    class Lib
    {
    }
}
