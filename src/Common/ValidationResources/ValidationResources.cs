// ContactLensTintController imports this namespace; nothing it calls lives here.
namespace Common.ValidationResources
{
}
