using System.Collections.Generic;

//宠物: 拥有的宠物和当前携带的宠物
[System.Serializable]
public class PetModule
{
    public int petID;
    public List<PetInfo> petList = new List<PetInfo>();

    public PetInfo petInfo
    {
        get { return petList.Find(p => p.id == petID); }
    }

    public bool HasPet(int id)
    {
        return petList.Exists(p => p.id == id);
    }

    public void Reset()
    {
        petID = 0;
        petList.Clear();
    }
}
