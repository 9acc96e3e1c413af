// Stand-in for the UnityEngine.Playables namespace: src only imports it; a type makes the namespace exist.
namespace UnityEngine.Playables
{
	public static class NamespacePlaceholder { }
}
