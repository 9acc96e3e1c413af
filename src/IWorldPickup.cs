using UnityEngine;

// Anything on the ground that players and bots can take: pickups and rideable dinosaurs.
public interface IWorldPickup
{
	Vector3 GetPosition();
	bool IsHidden();
	WorldPickup GetWorldPickup();
	WorldDinosaur GetWorldDinosaur();
}
