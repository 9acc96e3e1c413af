// Navigation groups; NavMeshHandler turns one into an area mask.
public enum E_NAV_GROUP { HUMAN, SMALL }
