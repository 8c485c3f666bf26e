// SunglassController imports this namespace; nothing it calls lives here.
namespace Common.Utils.Events
{
}
