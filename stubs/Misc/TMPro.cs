// Stand-in for the TMPro text namespace: src only imports it (`using TMPro;`); a type makes the namespace exist.
namespace TMPro
{
	public static class NamespacePlaceholder { }
}
