enum arcList_mode
{
    arc_none,
    arc_read,
    arc_write
}
