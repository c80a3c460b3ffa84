/*
 * Maps a CommandTypes value to a new instance of the matching AbstractCommand subclass. Callers
 * such as DBAccess choose how a statement runs by enum value, then set the command's sql,
 * connection and arguments themselves.
 */
namespace DatabaseDLL
{
    enum CommandTypes
    {
        QUERYCOMMAND,
        NOQUERYCOMMAND,
        SCALARCOMMAND,
        TRANSACTIONCOMMAND,
        STOREPROCEDURECOMMAND
    };

    class SimpleCommandFactory
    {
        public static AbstractCommand CreateCommand(CommandTypes type)
        {
            AbstractCommand abCommand = null;
            switch (type)
            {
                case CommandTypes.NOQUERYCOMMAND:
                    abCommand = new NoQueryCommand();
                    break;
                case CommandTypes.QUERYCOMMAND:
                    abCommand = new QueryCommand();
                    break;
                case CommandTypes.SCALARCOMMAND:
                    abCommand = new ScalarCommand();
                    break;
                case CommandTypes.TRANSACTIONCOMMAND:
                    abCommand = new TransactionCommand();
                    break;
                case CommandTypes.STOREPROCEDURECOMMAND:
                    abCommand = new StoreProcedureCommand();
                    break;
                // A value outside the five named members leaves abCommand null, so the caller
                // receives null rather than an exception.
                default:
                    break;
            }
            return abCommand;
        }
    }
}
