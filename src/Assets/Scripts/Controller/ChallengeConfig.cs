public class ChallengeConfig
{
}
