/*
 * Single-method command contract: Execute takes no arguments and returns nothing.
 */
namespace GALTENEX.Optimization.Tasks
{
    public interface ICommand
    {
        void Execute();
    }
}
