/*
 * Lists ways a CSV reader can treat an empty input line.
 */
namespace Mono.Csv {
    public enum EmptyLineBehavior {
        NoColumns = 0,
        EmptyColumn = 1,
        Ignore = 2,
        EndOfFile = 3,
    }
}
