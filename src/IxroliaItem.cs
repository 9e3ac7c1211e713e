namespace VelbeVio
{
    /// <summary>VelbeVio's behaviour on the scrap item that IxroliaRegistry builds.</summary>
    public class IxroliaItem : PhysicsProp
    {
    }
}
