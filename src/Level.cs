// The maps, stored in the room as ints; each scene is named like its value. 0-4 are the playable
// maps, AR is the tutorial room's map (loaded as MAP1).
public enum Level { MAP1, MAP2, MAP3, MAP4, BigIsland, AR }
