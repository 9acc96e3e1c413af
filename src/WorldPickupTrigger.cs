using System.Collections.Generic;
using UnityEngine;

// Trigger volume (a child of a pickup or dinosaur): registers the item with players who come
// near and deregisters it when they leave. Disable moves it out of reach while the item is hidden.
public class WorldPickupTrigger : MonoBehaviour
{
	readonly Dictionary<NetworkedPlayer, int> contacts = new Dictionary<NetworkedPlayer, int>();

	protected virtual void OnTriggerEnter(Collider other)
	{
		NetworkedPlayer player = PlayerOf(other);
		if (player == null)
			return;
		int count;
		contacts.TryGetValue(player, out count);
		contacts[player] = count + 1;
		if (count > 0)
			return;
		WorldPickup pickup = GetComponentInParent<WorldPickup>();
		WorldDinosaur dino = GetComponentInParent<WorldDinosaur>();
		if (pickup != null)
			pickup.RegisterWithPlayer(player);
		else if (dino != null)
			player.RegisterDinosaurForPrompt(dino);
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		NetworkedPlayer player = PlayerOf(other);
		int count;
		if (player == null || !contacts.TryGetValue(player, out count))
			return;
		if (count > 1)
		{
			contacts[player] = count - 1;
			return;
		}
		contacts.Remove(player);
		WorldPickup pickup = GetComponentInParent<WorldPickup>();
		WorldDinosaur dino = GetComponentInParent<WorldDinosaur>();
		if (pickup != null)
			pickup.DeregisterWithPlayer(player);
		else if (dino != null)
			player.DeregisterDinosaurForPrompt(dino);
	}

	static NetworkedPlayer PlayerOf(Collider other)
	{
		NetworkedPlayer player;
		ColliderDictionaryManager dictionary = ColliderDictionaryManager.Instance;
		return dictionary != null && dictionary.TryGet<NetworkedPlayer>(other, out player) ? player : null;
	}

	public void Enable()
	{
		transform.localPosition = Vector3.zero;
	}

	public void Disable()
	{
		transform.localPosition = Vector3.one * 1000f;
	}
}
