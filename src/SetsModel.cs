//JSON model for a Sets.json file (available sets and their metadata)
public class SetsModel {
	public int levelCount;
	public QuoteModel[] quotations;
}

public class QuoteModel {
	public string quote;
	public string author;
}
