namespace Windows
{
    class Web
    {
    }
}
