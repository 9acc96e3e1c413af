// The kinds of match; the first three index the event images, so they keep this order.
public enum GameType { SOLO, DUO, SQUAD, FFA, LAN, EXPERIENCED }
