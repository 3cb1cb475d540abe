namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Interface for abstract class AbstractProcess
    /// </summary>
    public partial interface IProcess
    {
    }
}
