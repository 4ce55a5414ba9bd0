/*
 * Two internal enums: one with two directions, one with three block-processing phases.
 */
namespace ChimaeraPlatform
{
    enum BlockchainTransportDirection { Forward, Rearward }
    enum BlockProcessPhase { Normal, FastForward, Rewind }
}
