// Why a reported player died.
public enum DeathReason { FRAG }
