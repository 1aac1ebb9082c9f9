public class WheelConfig
{
}
