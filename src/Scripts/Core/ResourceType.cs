public enum ResourceType
{
    Texture,
}
