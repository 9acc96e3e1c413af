public enum MenuType {
  START,
  CHARACTER,
  FRIENDS,
  MP_MATCH_OVER,
  // No menu open.
  COUNT
}
