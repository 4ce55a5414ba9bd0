/*
 * An internal enum of five states: Pending, Started, Halted, Completed and Failed.
 */
namespace ChimaeraPlatform
{
    enum TransportState { Pending, Started, Halted, Completed, Failed }
}
