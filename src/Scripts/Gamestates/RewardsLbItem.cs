// an entry of the rankings on the rewards screen
public class RewardsLbItem
{
    // the rankings of RankRewardDesc, by their index
    public static class RankingTypes
    {
        public const int INGAME = 0;
        public const int FRIENDS = 1;
    }
}
