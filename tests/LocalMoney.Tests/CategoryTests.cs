/*
 * Checks the endpoint that creates a category from a register entry. It answers 404 before any
 * document is open. Afterwards it returns the saved name as JSON, reuses Salary when the name
 * differs only in case and surrounding spaces, matches a parent name regardless of case, and
 * answers 400 for a parent that does not exist. The stored rows then confirm the revenue flag and
 * Bonus's parent.
 */
using System.Net;
using System.Net.Http.Json;
using LorsaLio.LocalMoney.Features.Data;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

public class CategoryTests
{
    [Fact]
    public async Task CreateCategoriesFromARegisterEntry()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/categories/createfromentry", Form(("Name", "Salary")))).StatusCode);
        await NewDocument(app, client);

        Assert.Equal("Salary", await Create(("Name", "Salary"), ("IsRevenue", "true")));
        Assert.Equal("Salary", await Create(("Name", " salary ")));
        Assert.Equal("Bonus", await Create(("Name", "Bonus"), ("ParentName", "SALARY")));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/categories/createfromentry", Form(("Name", "Fuel"), ("ParentName", "Car")))).StatusCode);

        var rows = data.GetCategoryListRows();
        Assert.True(rows.Single(row => row.Name == "Salary").IsRevenue);
        Assert.Equal(rows.Single(row => row.Name == "Salary").ID, rows.Single(row => row.Name == "Bonus").ParentCategoryID);

        async Task<string?> Create(params (string Key, string Value)[] fields)
        {
            var reply = await client.PostAsync("/categories/createfromentry", Form(fields));
            // Yields null when the reply's name field holds null.
            return (await reply.Content.ReadFromJsonAsync<Dictionary<string, object>>())!["name"]?.ToString();
        }
    }
}
