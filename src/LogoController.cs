/*
 * A Module with no handlers or state of its own.
 */
using Melvezo;

public class LogoController : Module
{
}
