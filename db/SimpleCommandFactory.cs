/*
 * Turns a CommandTypes value into a newly built command object of the matching kind, so callers
 * choose a command by enum value and never construct one themselves. Every call creates a separate
 * instance and never shares one.
 */
namespace db
{
    /// <summary>
    /// 命令工厂模式
    /// </summary>
    class SimpleCommandFactory
    {
        /// <summary>
        /// 创建一个命令对象
        /// </summary>
        /// <param name="type">命令的类型</param>
        /// <returns>类型对应的命令对象</returns>
        public static AbstractCommand CreateCommand(CommandTypes type)
        {
            // Held in one variable so that every case leaves the switch through the single return
            // below.
            AbstractCommand resultCommand = null;
            switch (type)
            {
                case CommandTypes.NOQUERYCOMMAND: resultCommand = new NoQueryCommand();
                    break;
                case CommandTypes.QUERYCOMMAND: resultCommand = new QueryCommand();
                    break; 
                case CommandTypes.SCALARCOMMAND: resultCommand = new ScalarCommand();
                    break;      
                case CommandTypes.TRANSACTIONCOMMAND: resultCommand = new TransactionCommand();
                    break;               
                case CommandTypes.STOREPROCEDURECOMMAND: resultCommand = new StoreProcedureCommand();
                    break;
            }
            // Returns null for a value that is not listed here.
            return resultCommand;
        }   
    }
}
