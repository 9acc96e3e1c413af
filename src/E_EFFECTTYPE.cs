// Index into EffectsManager's prefabs; also sent over RPCs as int.
public enum E_EFFECTTYPE { NONE, BULLET_LONG, BULLET_SHORT, PROJECTILE_LASERSHORT, IMPACT, EXPLOSION }
