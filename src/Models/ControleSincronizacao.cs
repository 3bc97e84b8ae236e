namespace PrinoZo.Models
{
        /// <summary>
        /// Controla a sincronização para cada terminal, 
        /// registrando as datas do último Upload e Download realizados.
        /// </summary>
    public class ControleSincronizacao
    {
        /// <summary>
        /// A new Id is generated on construction, so a row created in code has a key before it is
        /// saved.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Identificador único de cada cliente (gerado na instalação).
        /// </summary>
        public Guid TerminalId { get; set; }

        /// <summary>
        /// Última vez que o terminal realizou um UPLOAD bem-sucedido.
        /// </summary>
        public DateTime UltimaDataUpload { get; set; }

        /// <summary>
        /// Última vez que o terminal realizou um DOWNLOAD bem-sucedido.
        /// </summary>
        public DateTime UltimaDataDownload { get; set; }
    }
}
