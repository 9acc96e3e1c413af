// Dilophosaurs are not rideable; the others are.
public enum E_DINOTYPE { DILOPHOSAUR, RAPTOR }
