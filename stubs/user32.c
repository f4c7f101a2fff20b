/*
 * Stand-in for Windows' user32.dll under Mono: only GetCaretPos, which NativeMethods calls.
 * There is no native caret here, so it reports failure (FALSE) and ICDInputer places itself
 * at its own fallback point, just below the text box. Built by src/TorroLix.csproj off Windows.
 */
typedef struct
{
    int x;
    int y;
} POINT;

int GetCaretPos(POINT *lpPoint)
{
    (void)lpPoint;
    return 0;
}
