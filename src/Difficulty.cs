// The bots' skill, compared by order.
public enum Difficulty { EASY, MEDIUM, HARD, PRO }
