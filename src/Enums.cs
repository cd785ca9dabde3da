public enum E_DRIVE_STATUS
{
    SUCCESS = 0,
    ERROR
}

/// <summary>
/// Grade of a sample, in rising severity.
/// </summary>
internal enum E_INSPEC_RESULT
{
    e_INSPEC_RESULT_NONE,
    e_INSPEC_RESULT_GREEN,
    e_INSPEC_RESULT_ORANGE,
    e_INSPEC_RESULT_RED
}

internal enum E_INSPEC_THREAD_RESULT
{
    e_INSPEC_THREAD_RESULT_SUCCESS,
    e_INSPEC_THREAD_RESULT_NO_DISC,
    e_INSPEC_THREAD_RESULT_STOP_REQUESTED
}

public enum E_SPEED
{
    E_SPEED_NORMAL,
    E_SPEED_HIGH
}
