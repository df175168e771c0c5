// Stand-in for the GAF animation plug-in: the game imports its namespaces and uses none of its types.
namespace GAF
{
}

namespace GAF.Assets
{
}
