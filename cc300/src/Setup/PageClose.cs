/*
 * Declares the parameterless callback type a page raises when it closes; Edit's close event uses
 * it.
 */
namespace cc300.Setup
{
    public delegate void PageClose();
}
