namespace pelvatra.Core.Services.Sharing
{
    // Serializes an enum value as {"value":"NAME"}, the form the Facebook API takes.
    public class EnumHolder<T>
    {
        /// <summary>
        /// ToString sends the enum member name, not its numeric value.
        /// </summary>
        public EnumHolder(T value)
        {
            this.value = value.ToString();
        }

        public string value { get; private set; }
    }
}
