/*
 * Three display states: ICD tree, search list, or neither.
 */
namespace TorroLix.ICDLib
{
    enum ICDViewMode
    {
        ICDTree = 0,
        SearchList = 1,
        None = 2
    }
}
