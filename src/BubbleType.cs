/// <summary>
/// The three kinds of unrest; each has its own bar and material.
/// </summary>
public enum BubbleType
{
    Type1 = 1,
    Type2 = 2,
    Type3 = 3,
}
