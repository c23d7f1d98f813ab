// Stands in for the sign-in plug-in's REST helper namespace, which MenuHome imports but does not use.
namespace P31.RestKit
{
	// Placeholder only: a C# namespace exists through a type in it.
	internal class Placeholder
	{
	}
}
