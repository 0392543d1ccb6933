/*
 * Example caller: stores a loan application as a reference, updates it, prints its history,
 * starts a case for it on the engine and prints the pending cases. Reads the same settings as the
 * library: CAMUNDA_CONNECTION_STRING, CAMUNDA_DB_NAME, CAMUNDA_URL, CAMUNDA_USER and
 * CAMUNDA_PASSWORD.
 */
using System;
using System.Collections.Generic;
using DorleTor.Camunda.Infrastructures.Contracts;
using DorleTor.Camunda.Infrastructures.Serivces;
using Example;

var context = new CamundaContext(new CamundaDbBuilder());
var service = new CamundaService<LoanApplication>(context, context);

var code = await service.CreateRef(new LoanApplication { Borrower = "Ann Lee", Amount = 10000 });
Console.WriteLine($"created reference {code}");

await service.UpdateRef(code, new LoanApplication { Borrower = "Ann Lee", Amount = 12000 });
foreach (var history in await service.GetHistoriesByRefCode(code))
{
    foreach (var change in history.Changes)
    {
        Console.WriteLine($"history {history.Code}: {change.Name} {change.Old} -> {change.New}");
    }
}

await service.StartCase("loan-approval", new Dictionary<string, object> { ["refCode"] = code, ["amount"] = 12000 });

var pending = await service.GetPendingCasePageByExpression(null, 1);
Console.WriteLine($"pending cases: {pending.Count}");
foreach (var @case in pending.Models)
{
    Console.WriteLine($"{@case.Code} {@case.ProcessDefCode} {@case.Reference?.Document.Borrower}");
}
