// The story's namespace (PlanetContext uses it); none of its members are called yet.
namespace Narration
{
}
