// Codes of our own failures for the join-fail prompt (Photon's own codes are in the 32000s).
public enum JoinFail { FailedToSpawn = 1 }
