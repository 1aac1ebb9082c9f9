public class PetInfo
{
    public int id;
}
