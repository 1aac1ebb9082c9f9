public enum ItemID
{
    CrystalStone = 1,
    GlyphsDust = 2,
    GuildSignet = 3,
    GeneralChip = 5,
    Rename = 7,
    FriendQuota = 8,
    HeroCard = 30,
    Essence = 31,
    GLORYS_SIGNET = 50,
    Energy = 51,
    EquipmentTicket = 53,
    GlyphsTicketEx = 54,
    GlyphsTicket = 55,
    TroopsCard = 57,
}
