// the powerups which are charged per race, by their slot in the save game
public class PowerUpCards
{
    public enum POWERUP_TYPES { BOMB = 0, BOOST, MAGNET };
}
