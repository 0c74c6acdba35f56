/*
 * Lists three causes an initialisation can be attributed to: laser activation, a laser change and
 * a visibility change.
 */
namespace TalnoTec.Views
{
    internal enum eInitBy
    {
        LaserActivate,
        LaserChange,
        VisibleChange
    }
}
