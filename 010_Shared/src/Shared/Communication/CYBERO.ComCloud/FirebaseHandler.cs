namespace CYBERO.ComCloud
{
}
