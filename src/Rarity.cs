// Item rarity, ordered; COUNT is the "none/any" sentinel.
public enum Rarity { COMMON, UNCOMMON, RARE, COUNT }
