namespace SelroTro.Ogolne.Abstractions.Commands
{
    /// <summary>Runs one command; results, if any, are written back into the command.</summary>
    public interface ICommandHandler<in TCommand>
    {
        void Handle(TCommand command);
    }
}
