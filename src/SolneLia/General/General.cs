// The namespace SourcesController imports; it holds no types of its own yet.
namespace SolneLia.General
{
}
