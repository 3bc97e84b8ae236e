/*
 * Plain class holding one change record: table, action and record id as strings, with DadosAntes
 * nullable but DadosDepois not.
 */
using System;

namespace PrinoZo.Models;

public class LogAlteracoes
{
    public Guid Id { get; set; }
    public string TabelaAlterada { get; set; } = null!;
    public string Acao { get; set; } = null!;
    public string RegistroId { get; set; } = null!;
    public string? DadosAntes { get; set; }
    public string DadosDepois { get; set; } = null!;
    public string? Usuario { get; set; }
    public DateTime DataAlteracao { get; set; }
}
