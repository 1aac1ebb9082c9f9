// Stand-in for the app store's in-app review prompt behind the game's MobileRating: there is no store on this
// machine, so no prompt is shown.
public static class StoreReview
{
    public static void Request()
    {
    }
}
