namespace DanceWizard
{
}
