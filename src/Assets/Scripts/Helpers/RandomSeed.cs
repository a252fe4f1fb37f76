// Repeatable random numbers from a seed.
public class RandomSeed
{
    private readonly System.Random _random;

    public RandomSeed(int seed)
    {
        _random = new System.Random(seed);
    }

    // min inclusive, max exclusive.
    public int getIntInRange(int min, int max)
    {
        return _random.Next(min, max);
    }
}
