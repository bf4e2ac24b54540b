// Stand-in for the platform's web API server; see README.
public static class Program
{
    public static int Main(string[] args) => 0;
}
