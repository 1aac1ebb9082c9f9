// 应用商店评分提示
public static class MobileRating
{
    public static void Check()
    {
        StoreReview.Request();
    }
}
